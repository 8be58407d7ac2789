/*
 * Adds a top-bar button, shown only for the EvrevelCharacter, that toggles the CG gallery screen
 * open or closed; its open state is read straight from the gallery screen.
 */
using STS2RitsuLib.TopBar;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.UI
{
    [RegisterOwnedTopBarButton("cgreview",
        IconPath = "res://EVREVEL/ui/cgreview.png",
        ButtonOrder = 10)]
    public class CgreviewButtonHandler : IModTopBarButtonHandler
    {
        public void OnClick(ModTopBarButtonContext ctx)
        {
            if (NCgGalleryScreen.IsOpen)
            {
                NCgGalleryScreen.Close();
            }
            else
            {
                NCgGalleryScreen.Open();
            }
        }

        public bool IsVisible(ModTopBarButtonContext ctx)
        {
            // Shown only for the EvrevelCharacter; a null player hides it.
            return ctx.Player?.Character is EvrevelCharacter;
        }

        public bool IsOpen(ModTopBarButtonContext ctx)
        {
            return NCgGalleryScreen.IsOpen;
        }

        public int GetCount(ModTopBarButtonContext ctx)
        {
            // Returns -1 for every context, whatever the player or gallery state.
            return -1;
        }
    }
}
