using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// One HTTP request, sent as soon as it is created. A coroutine yields on Wait() until it ends, at
/// least one frame as an engine web request does, so an answer is never handled in the frame that sent
/// it; then either exception holds what stopped it, or response holds the HTTP status, the body and the
/// response headers.
/// </summary>
public class HLNetHTTPRequest
{
	public class Response
	{
		public int status;
		public string text;
		public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	public const int TimeoutSeconds = 30;

	private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(TimeoutSeconds) };

	private Task m_task;

	public Exception exception;
	public Response response;

	public bool isDone
	{
		get { return m_task.IsCompleted; }
	}

	public static HLNetHTTPRequest CreatePostRequest(string url, string body, Dictionary<string, string> headers)
	{
		HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url);
		message.Content = new StringContent(body, Encoding.UTF8, "application/json");
		return new HLNetHTTPRequest(message, headers);
	}

	public static HLNetHTTPRequest CreateGetRequest(string url, Dictionary<string, string> headers)
	{
		return new HLNetHTTPRequest(new HttpRequestMessage(HttpMethod.Get, url), headers);
	}

	private HLNetHTTPRequest(HttpRequestMessage message, Dictionary<string, string> headers)
	{
		foreach (KeyValuePair<string, string> header in headers)
		{
			message.Headers.TryAddWithoutValidation(header.Key, header.Value);
		}
		m_task = Send(message);
	}

	public IEnumerator Wait()
	{
		do
		{
			yield return null;
		}
		while (!m_task.IsCompleted);
	}

	private async Task Send(HttpRequestMessage message)
	{
		try
		{
			using (HttpResponseMessage httpResponse = await s_client.SendAsync(message).ConfigureAwait(false))
			{
				Response result = new Response();
				result.status = (int)httpResponse.StatusCode;
				result.text = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
				foreach (KeyValuePair<string, IEnumerable<string>> header in httpResponse.Headers)
				{
					result.headers[header.Key] = string.Join(",", header.Value);
				}
				response = result;
			}
		}
		catch (Exception e)
		{
			exception = e;
		}
		finally
		{
			message.Dispose();
		}
	}
}
