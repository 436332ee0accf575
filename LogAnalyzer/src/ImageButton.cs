using System.Windows.Controls;

namespace LogAnalyzer
{
    /// <summary>
    /// The title bars' and tool bars' picture buttons; the pictures are not part of this build, so
    /// it is a plain button.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
