/*
 * Declares MenuAction, a delegate type for methods taking no arguments and returning nothing.
 */
namespace Screens
{

    public delegate void MenuAction();


}
