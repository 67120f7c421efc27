using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
    Text text;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        float fps;
        // Frame rate is the reciprocal of the last frame time, e.g. 0.016 s gives 62.5; a zero
        // deltaTime gives Infinity.
        fps = 1 / Time.deltaTime;
        // Shows the unrounded value, so the readout changes every frame.
        text.text = fps.ToString();
    }
}
