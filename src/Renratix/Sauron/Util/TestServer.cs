/*
 * Fakes a server for tests: each call to PrepareResponse records the request and returns the next
 * canned response in the order given. SimulateCoroutine runs a flattened coroutine to completion
 * synchronously.
 */
using System.Collections;
using System.Collections.Generic;

using Renratix.Config;
using Renratix.Util;
using Renratix.Testing;
using Renratix.Analytics;

namespace Renratix.Sauron.Util
{
	public class TestServer
	{
		TestResponse[] Responses;
		protected TestServer()
		{
			Requests = new List<TestRequest>();
		}
		public TestServer(params TestResponse[] responses)
		{
			Responses = responses;
			Requests = new List<TestRequest>();
		}
		public List<TestRequest> Requests { get; private set; }
		public virtual TestResponse PrepareResponse(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Requests.Add(new TestRequest(url, postData, headers));
			// The request is added first, so Requests.Count - 1 is this call's zero-based index;
			// with two responses, the third call gets the "Out of responses" reply instead.
			if (Responses.Length > Requests.Count - 1) {
				return Responses[Requests.Count - 1];
			} else {
				return new TestResponse(null, "Out of responses", null);
			}
		}
		public void SimulateCoroutine(IEnumerator enumerator)
		{
			enumerator = enumerator.FlattenCoroutine();
			while (enumerator.MoveNext()) ;
		}
	}
}
