/*
 * Shared response envelopes and channels. ResponseApi carries success, message, exception text and
 * a timestamp, and the generic subclasses add a single Data value or a Data list with totals.
 * DTOChannels bundles three unbounded channels, for webview requests, webview responses and
 * Baileys responses.
 */
using System.Threading.Channels;
using PelviVia.app.shared.VM;

namespace PelviVia.app.shared.DTO.DTOGeneric
{
    public class ResponseApi
    {
        public string Message { get; set; } = string.Empty;
        public string Exception { get; set; } = string.Empty;
        /// <summary>
        /// Set from local DateTime.Now when the object is built, not when it is sent.
        /// </summary>
        public DateTime DateResponse { get; set; } = DateTime.Now;
        public ResponseApi()
        {

        }
        public bool IsSuccess { get; set; }
    }

    public class ResponseApiWithData<T> : ResponseApi
    {
        public ResponseApiWithData(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }

    public class ResponseApiWithListData<T> : ResponseApi
    {
        public ResponseApiWithListData(List<T> data)
        {
            Data = data;
        }

        /// <summary>
        /// Starts Data as an empty list, while Total and TotalRecords stay 0 until set.
        /// </summary>
        public ResponseApiWithListData()
        {
            Data = new List<T>();
        }

        public List<T> Data { get; set; }
        public int Total { get; set; }
        public int TotalRecords { get; set; }
    }

    public class DTOChannels
    {
        /// <summary>
        /// Unbounded channels never make a writer wait, so queued items grow without limit if
        /// readers lag. Each DTOChannels instance owns its own three channels, so writers and
        /// readers must share one instance.
        /// </summary>
        public Channel<DTOWebview.DTOApiRequest> channelApiRequest = Channel.CreateUnbounded<DTOWebview.DTOApiRequest>();
        public Channel<DTOWebview.DTOApiResponse> channelApiResponse = Channel.CreateUnbounded<DTOWebview.DTOApiResponse>();


        public Channel<DTOBaileys.DTOResponse> channelBaileysResponse = Channel.CreateUnbounded<DTOBaileys.DTOResponse>();
    }

    /// <summary>
    /// Sort direction of the lists' int SortOrder: 1 reads ascending.
    /// </summary>
    public static class OrderType
    {
        public const int Asc = 1;
    }
}
