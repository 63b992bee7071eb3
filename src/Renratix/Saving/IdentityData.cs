/*
 * Holds an optional provider, ID and identity name, all three printed by ToString.
 */
using System;

namespace Renratix.Saving
{
    [Serializable]
    public class IdentityData
    {
        [Optional]
        public string Provider;

        [Optional]
        public string ID;

        [Optional]
        public string IdentityName;

        public override string ToString()
        {
            return string.Format("[IdentityData: Provider={0}, ID={1}, IdentityName={2}]", Provider, ID,  IdentityName);
        }
    }
}
