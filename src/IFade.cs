/*
 * Declares one interface whose only member is a float property, Range, that implementers must let
 * callers get and set.
 */
using System;
using UnityEngine;

public
interface IFade {
	float Range { get; set; }
}
