/*
 * A PictureBox whose double buffering starts off and can be switched at run time through
 * SetDoubleBuffered.
 */
using System.Windows.Forms;
using SlimDX.Direct3D9;

namespace SDXLib
{
    public class SingleBufferedPictureBox : PictureBox
    {
        public void SetDoubleBuffered(bool flag)
        {
            this.DoubleBuffered = flag;
        }

        public SingleBufferedPictureBox()
        {
            this.DoubleBuffered = false;
        }
    
    }
}
