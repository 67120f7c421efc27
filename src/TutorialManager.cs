/*
 * Shows the tutorial panel for a stage and hides all panels again. OnTutorial adds one to
 * stage_id, so ids 0 to 4 show panels 1 to 5, and ids 12, 13, 19, 20, 26 and 33 show panels 13,
 * 14, 20, 21, 27 and 34; any other id shows nothing. Earlier panels are not hidden here.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour {

	public GameObject tutorial_1;	//説明_1
	public GameObject tutorial_2;	//説明_2
	public GameObject tutorial_3;	//説明_3
	public GameObject tutorial_4;	//説明_4
	public GameObject tutorial_5;	//説明_5
	public GameObject tutorial_13;	//説明_13
	public GameObject tutorial_14;	//説明_14
	public GameObject tutorial_20;	//説明_20
	public GameObject tutorial_21;	//説明_21
    public GameObject tutorial_27;  //説明_27
	public GameObject tutorial_34;  //説明_34

	//====================//
	// チュートリアルの制御 //
	//====================//
	public void OnTutorial(long stage_id) {

        stage_id++;

		if (1 <= stage_id && stage_id <= 5)
        {   //stage_id == 1 ~ 5
			// The switch subtracts one again, so case 0 is stage 1.
			switch (stage_id - 1) {
			case 0:	//ステージ1
				tutorial_1.SetActive (true);
				break;
			case 1:	//ステージ2
				tutorial_2.SetActive (true);
				break;
			case 2:	//ステージ3
				tutorial_3.SetActive (true);
				break;
			case 3:	//ステージ4
				tutorial_4.SetActive (true);
				break;
			case 4:	//ステージ5
				tutorial_5.SetActive (true);
				break;
			default:	//ないよ
				break;
			}
		}
		else if(stage_id == 13)
        {   //ステージ13
			tutorial_13.SetActive (true);
		}
		else if(stage_id == 14)
        {   //ステージ14
			tutorial_14.SetActive (true);
		}
		else if(stage_id == 20)
        {   //ステージ20
			tutorial_20.SetActive (true);
        }
        else if (stage_id == 21)
        {   //ステージ21
            tutorial_21.SetActive(true);
        }
        else if (stage_id == 27)
        {   //ステージ27
            tutorial_27.SetActive(true);
        }
        else if (stage_id == 34)
        {   //ステージ34
            tutorial_34.SetActive(true);
        }
	}

	public void endTutorial() {

		// Every panel field must be assigned, or this throws before the remaining panels are
		// hidden.
		tutorial_1.SetActive (false);
		tutorial_2.SetActive (false);
		tutorial_3.SetActive (false);
		tutorial_4.SetActive (false);
		tutorial_5.SetActive (false);
		tutorial_13.SetActive (false);
		tutorial_14.SetActive (false);
		tutorial_20.SetActive (false);
        tutorial_21.SetActive(false);
        tutorial_27.SetActive(false);
        tutorial_34.SetActive(false);
    }
}
