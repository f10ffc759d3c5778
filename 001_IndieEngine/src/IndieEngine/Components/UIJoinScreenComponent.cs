/*
 * Declares an internal class that has no members or behaviour.
 */
namespace IndieEngine.IndieEngine.Components
{
    class UIJoinScreenComponent
    {
    }
}
