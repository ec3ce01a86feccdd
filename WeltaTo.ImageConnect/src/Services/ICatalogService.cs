/*
 * Asynchronous contract for fetching the list of basic product names as strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WeltaTo.ImageConnect.Services
{
    public interface ICatalogService
    {
        Task<List<string>> GetBasicProducts();
    }
}
