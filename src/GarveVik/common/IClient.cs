/*
 * Contract for clients whose service connection can be closed on request.
 */
namespace GarveVik.common
{
    public interface IClient
    {
        void Disconnect();
    }
}
