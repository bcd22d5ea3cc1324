/*
 * Defines what an item must provide: starting against a shared dictionary path, sized tile and
 * focus controls, and height limits.
 */
using MeldaRel.Networking;
using System.Windows.Forms;
using System.Drawing;

namespace SideItem
{
    public interface IItem
    {
        void StartItem(MeldaRel.Networking.SharedDictionary sd, string path, bool master);

        void StopItem();

        Control GetTile(Size size);

        Control GetTransientFocus(Size size);

        void SeparateItem();

        int MaxHeight();

        int MinHeight();

        void SetWidth(int width);
    }
}
