/*
 * Button that exposes its control Name through INamedItem, reading and writing the same property.
 */
using System.Windows.Forms;

internal class NamedButton : Button, INamedItem
{
    // Properties
    string INamedItem.Name
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }
}
