// Stand-in for the GalsaVio SNTP client: offline, so every query completes on a pool thread with
// Succeeded=false and a per-server failure count; SkipServer set by a handler moves on to the next server.
using System;
using System.Threading;
using GalsaVio.Components.SNTP;

namespace GalsaVio.Components {
  public class SNTPClient {
    readonly RemoteSNTPServer[] servers;
    int serverIndex;
    int failureCount;

    public SNTPClient(string[] hostNamesOrAddresses) {
      servers = new RemoteSNTPServer[hostNamesOrAddresses.Length];
      for (int i = 0; i < servers.Length; i++)
        servers[i] = new RemoteSNTPServer(hostNamesOrAddresses[i]);
    }

    public event EventHandler<QueryServerCompletedEventArgs> QueryServerCompleted;

    public void QueryServerAsync() {
      ThreadPool.QueueUserWorkItem(delegate { Query(); });
    }

    void Query() {
      QueryServerCompletedEventArgs e = new QueryServerCompletedEventArgs();
      RemoteSNTPServer server;
      lock (servers) {
        server = servers[serverIndex];
        e.FailureCount = ++failureCount;
      }
      // No network here: the name never resolves.
      e.ErrorData = new ErrorData("Could not resolve host " + server);
      e.Succeeded = false;

      EventHandler<QueryServerCompletedEventArgs> handler = QueryServerCompleted;
      if (handler != null)
        handler(this, e);

      if (e.SkipServer) {
        lock (servers) {
          serverIndex = (serverIndex + 1) % servers.Length;
          failureCount = 0;
        }
      }
    }
  }
}
