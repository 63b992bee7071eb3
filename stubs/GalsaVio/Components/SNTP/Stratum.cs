// Stand-in for the GalsaVio SNTP client's Stratum: how far the answering server is from a reference clock.
namespace GalsaVio.Components.SNTP {
  public enum Stratum {
    Unspecified,
    Primary,
    Secondary
  }
}
