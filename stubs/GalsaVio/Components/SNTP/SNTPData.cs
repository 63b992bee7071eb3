// Stand-in for the GalsaVio SNTP client's SNTPData: the parts of a server answer the game reads; offline
// none is ever made.
namespace GalsaVio.Components.SNTP {
  public class SNTPData {
    /// <summary>Seconds to add to the local clock.</summary>
    public double LocalClockOffset { get; internal set; }
    public Stratum Stratum { get; internal set; }
  }
}
