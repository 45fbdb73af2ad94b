/*
 * Declares asynchronous GET and POST calls that return a typed WebServiceResult for a named
 * action.
 */
using System.Threading.Tasks;

namespace rentaLix.ServiceConfiguration
{
    public interface IWebService
    {
        Task<WebServiceResult<T>> PostAsync<T>(string action, string objectdata, bool IsTackUrl);

        Task<WebServiceResult<T>> GetAsync<T>(string action, string objectdata, bool IsTackUrl);
    }
}
