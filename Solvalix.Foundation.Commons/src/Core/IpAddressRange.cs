using System.Net;

namespace Solvalix.Foundation.Commons.Core
{
    /// <summary>
    /// An inclusive range of IP addresses of one family (IPv4 or IPv6).
    /// </summary>
    public class IpAddressRange
    {
        private readonly byte[] _lower;
        private readonly byte[] _upper;
        private readonly System.Net.Sockets.AddressFamily _family;

        public IpAddressRange(IPAddress lower, IPAddress upper)
        {
            _family = lower.AddressFamily;
            _lower = lower.GetAddressBytes();
            _upper = upper.GetAddressBytes();
        }

        /// <summary>
        /// True when the address lies between the bounds, both included; an address of the other
        /// family is never in range.
        /// </summary>
        public bool IsInRange(IPAddress address)
        {
            if (address == null || address.AddressFamily != _family)
            {
                return false;
            }

            var bytes = address.GetAddressBytes();

            return Compare(bytes, _lower) >= 0 && Compare(bytes, _upper) <= 0;
        }

        private static int Compare(byte[] left, byte[] right)
        {
            for (int i = 0; i < left.Length && i < right.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return left[i] < right[i] ? -1 : 1;
                }
            }

            return 0;
        }
    }
}
