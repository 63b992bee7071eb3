/*
 * Supporting types for an SNTP query. ErrorData records whether a failure happened, along with its
 * message and any exception. The completion event args carry the data, a success flag, a failure
 * count and a writable skip flag. RemoteSNTPServer holds a host and port and resolves them to an
 * endpoint.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Net;

namespace GalsaVio.Components.SNTP {
  public class ErrorData {
    // Internal members
    internal ErrorData(string errorText) {
      ErrorText = errorText;
      Error = true;
    }

    internal ErrorData(Exception exception) {
      ErrorText = exception.Message; Exception = exception;
      Error = true;
    }

    /// <summary>
    /// Leaves Error false and both text and exception null: the no-error state that the event args
    /// start with.
    /// </summary>
    internal ErrorData() { }

    public bool Error { get; private set; }
    public string ErrorText { get; private set; }
    public Exception Exception { get; private set; }
  }

  public class QueryServerCompletedEventArgs : EventArgs {
    // Internal constructor
    internal QueryServerCompletedEventArgs() {
      ErrorData = new ErrorData();
    }

    public SNTPData Data { get; internal set; }
    public ErrorData ErrorData { get; internal set; }
    public bool Succeeded { get; internal set; }
    public int FailureCount { get; internal set; }
    // Extra property for continuing the query with the next server in the list.
    public bool SkipServer { get; set; }
  }

  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class RemoteSNTPServer {
    public const int DefaultPort = 123;

    public RemoteSNTPServer(string hostNameOrAddress, ushort port) {
      HostNameOrAddress = hostNameOrAddress; Port = port;
    }

    public RemoteSNTPServer(string hostNameOrAddress) : this(hostNameOrAddress, DefaultPort) { }

    string _HostNameOrAddress;

    public string HostNameOrAddress {
      get { return _HostNameOrAddress; }
      // Trim makes a null value throw, and stops surrounding spaces from ever reaching DNS.
      set { _HostNameOrAddress = value.Trim(); }
    }

    [Description("The port number that this server uses.")]
    [DefaultValue(DefaultPort)]
    [NotifyParentProperty(true)]
    public ushort Port { get; set; }

    public IPEndPoint GetIPEndPoint() {
      // Resolves on every call and takes the first returned address, which may be IPv4 or IPv6.
      return new IPEndPoint(Dns.GetHostAddresses(HostNameOrAddress)[0], Port);
    }

    public override string ToString() {
      return string.Format("{0}:{1}", HostNameOrAddress, Port);
    }
  }
}
