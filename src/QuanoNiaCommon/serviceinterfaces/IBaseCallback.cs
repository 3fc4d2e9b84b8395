/*
 * Marks a client-side object that the agent service calls back. The callback clients share no
 * member, so it has none.
 */
namespace QuanoNiaCommon.serviceinterfaces
{
    public interface IBaseCallback
    {
    }
}
