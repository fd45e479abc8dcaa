/*
 * A callback that builds and returns a tutorial's argument array when it is invoked.
 */
namespace Tutorials
{
    public delegate object[] TutorialParamsGenerator();
}
