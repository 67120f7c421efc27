using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the battle (GameMain), its prefabs, the result, retire and tutorial windows
    public partial class World
    {
        void BuildBattle()
        {
        }

        void LinkBattle()
        {
        }
    }
}
