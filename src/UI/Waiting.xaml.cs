/*
 * Code-behind for a control whose markup spins a gray arc once per second forever; the constructor
 * only loads that markup.
 */
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Represents a <see cref="UserControl"/> that displays an animation for a waiting period.
    /// </summary>
    public partial class Waiting : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Waiting"/> class.
        /// </summary>
        public Waiting()
        {
            this.InitializeComponent();
        }
    }
}
