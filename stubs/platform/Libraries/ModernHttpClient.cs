// Stands in for ModernHttpClient's NativeMessageHandler (Android's native HTTP stack): the
// framework's HttpClientHandler does the work.
using System.Net.Http;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
	}
}
