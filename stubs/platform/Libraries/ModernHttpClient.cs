// Stands in for ModernHttpClient's NativeMessageHandler (Android's native HTTP stack): the
// framework's HttpClientHandler does the work. Like the native stack, a server that can't be
// reached fails with the socket's or the web request's own exception.
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			try
			{
				return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}
			catch (HttpRequestException e) when (e.InnerException is WebException || e.InnerException is SocketException)
			{
				throw e.InnerException;
			}
		}
	}
}
