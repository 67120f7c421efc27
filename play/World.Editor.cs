using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the map editor
    public partial class World
    {
        void BuildEditor()
        {
        }

        void LinkEditor()
        {
        }
    }
}
