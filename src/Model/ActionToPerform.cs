/*
 * Three kinds of change that code can act on: add, delete and rename.
 */
namespace Garlerel.Model
{
    public enum ActionToPerform
    {
        Add,
        Delete,
        Rename
    }
}
