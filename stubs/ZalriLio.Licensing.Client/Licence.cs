// Stand-in for the maker's licensing client ZalriLio.Licensing.Client. It stands in for a licence
// server that holds no licence for this product: every answer is "not activated, trial expired",
// whatever is asked. Nothing can change that: the answers are fixed and
// there is no way to set them.
namespace ZalriLio.Licensing.Client
{
    /// <summary>The state of a product's trial period.</summary>
    public enum TrialStatus
    {
        /// <summary>The trial is running and the product is in use under it.</summary>
        InUse,
        /// <summary>The trial has not expired.</summary>
        NotExpired,
        /// <summary>The trial has ended.</summary>
        Expired
    }

    /// <summary>The licence the licence server answers for a product.</summary>
    public sealed class Licence
    {
        private Licence()
        {
        }

        /// <summary>
        /// Asks for the licence of a product (its number, name, major and minor version, and the
        /// caller's licence data name). No licence is ever held: the answer is always an
        /// unactivated licence whose trial has expired, with no serial number and no edition.
        /// </summary>
        public static Licence GetLicence(int productId, string productName, int majorVersion, int minorVersion, string licenceDataName)
        {
            return new Licence();
        }

        /// <summary>Whether the product has been activated with a serial number.</summary>
        public bool Activated { get { return false; } }

        /// <summary>The state of the trial.</summary>
        public TrialStatus TrialStatus { get { return TrialStatus.Expired; } }

        /// <summary>The serial number the product was activated with; null when not activated.</summary>
        public string SerialNumber { get { return null; } }

        /// <summary>The licensed edition; null when not activated.</summary>
        public string Edition { get { return null; } }
    }
}
