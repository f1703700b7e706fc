/*
 * Empty class with only a parameterless constructor and no state.
 */
using System.Windows.Forms;

namespace VIO
{
    class menu
    {
        public menu()
        {
        }
    }
}
