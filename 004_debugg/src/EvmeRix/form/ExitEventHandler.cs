/*
 * Declares a delegate type that takes no arguments and returns nothing, named for exit events.
 */
namespace EvmeRix.form
{
    public delegate void ExitEventHandler();
}
