/*
 * Extension helpers that print any object, including null, as text, and test whether a string
 * begins with a vowel.
 */
using System;

namespace Renratix.Util {
  public static class StringUtil {
    public static string SafeToString(this object obj) {
      if (obj == null) {
        return "null";
      }
      return obj.ToString();
    }

    public static string ToStringInvariant(this object self) {
      if (self == null) { return "null"; }
      if (self is IFormattable) {
        // Uses the general format and the invariant culture, so 1.5 prints as "1.5" whatever the
        // current culture.
        return ((IFormattable)self).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
      }

      return self.ToString();
    }

    public static bool StartsWithVowel(this string value) {
      if (string.IsNullOrEmpty(value)) {
        return false;
      }

      char c = char.ToLowerInvariant(value[0]);
      return c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u';
    }
  }
}
