using System.Windows.Forms;

namespace VIO
{
    static class Program
    {
        /// <summary>
        /// The start of VIO: runs the main form.
        /// </summary>
        static void Main()
        {
            Application.Run(new VIO());
        }
    }
}
