/*
 * A menu item has editable Text and a method that is called when it is tapped.
 */
namespace MivoTro.Controls
{
    public interface ICustomMenuItem
    {
        string Text { get; set; }

        void OnTapped();
    }
}
