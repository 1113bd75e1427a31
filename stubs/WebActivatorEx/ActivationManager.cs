// Placeholder for WebActivatorEx (not served by any package registry), written for this code base.
// The callers import the namespace but use none of its types; a using of a namespace needs one
// type in it to compile, and this is that type.

namespace WebActivatorEx
{
    public static class ActivationManager
    {
    }
}
