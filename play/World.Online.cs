using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the shared maps screen
    public partial class World
    {
        void BuildOnline()
        {
        }

        void LinkOnline()
        {
        }
    }
}
