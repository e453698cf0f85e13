// Part of the phone stand-in: its network. Requests to the data web service go to the address
// that the device's settings name (the TransitServer), path and query kept; with the network
// switched off they fail as they would on the phone.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Device
{
    public class Network : DelegatingHandler
    {
        readonly Uri _dataService;

        public Network(Uri dataService) : base(new HttpClientHandler())
        {
            _dataService = dataService;
        }

        public bool IsOn { get; set; } = true;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!IsOn)
                throw new HttpRequestException("No network connection.");
            request.RequestUri = new Uri(_dataService, request.RequestUri.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
