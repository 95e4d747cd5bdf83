// Stand-in for I2 Localization's LocalizedString, not the real thing: no language sources, so a term reads as itself.
using System;

namespace I2.Loc
{
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public static implicit operator string(LocalizedString s) => s.mTerm;

        public override string ToString() => mTerm;
    }
}
