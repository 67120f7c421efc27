using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the title screen with its windows, the stage select and the stage detail
    public partial class World
    {
        void BuildTitle()
        {
        }

        void LinkTitle()
        {
        }
    }
}
