using UnityEngine;
using Amazon;
using Amazon.CognitoIdentity;

/// <summary>
/// Start and Update are empty, so attaching this component has no effect at runtime.
/// </summary>
public class getIdentityID : MonoBehaviour {

	// Use this for initialization
	void Start () {

    }

	// Update is called once per frame
	void Update () {
		
	}

}
