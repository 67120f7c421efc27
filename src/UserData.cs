/*
 * Static fields hold the current user's identity for the whole process.
 */
using UnityEngine;

public class UserData
{
	public static string unique_id;
	public static string user_name;
    public static string user_id;
}
