/*
 * Shared tile words together with the per-frame maps whose entries index into them.
 */
using System.Collections.Generic;

namespace ImageConverter.Converter.CharSetConverters.Result
{
    public class CharSetWithBgMaps : BaseCharSet
    {
        public IList<BgMap> BgMaps { get; }

        public CharSetWithBgMaps(ushort[] data, string name, IList<BgMap> bgMaps) : base(data, name)
        {
            BgMaps = bgMaps;
        }
    }
}
