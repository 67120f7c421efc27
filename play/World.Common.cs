using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the common objects (camera, canvas, GameManager, TextData, SpriteData, MapChipMasterData, ColorData, FadeOut, admob, DBManager, ShareManager)
    public partial class World
    {
        void BuildCommon()
        {
        }

        void LinkCommon()
        {
        }
    }
}
