/*
 * A SelItemContainer subtype that adds nothing beyond the base behaviour.
 */
namespace Menu
{
    class SpinItemContainer : Tools.SelItemContainer
    {
        public SpinItemContainer() : base()
        {
        }
    }
}
