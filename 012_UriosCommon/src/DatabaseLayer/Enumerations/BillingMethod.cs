/*
 * A fixed set of three instances, each with a display name. The private constructor stops any
 * others from being made, and without an Equals override two values compare by reference.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// How a relation receives its invoices.
    /// </summary>
    public sealed class BillingMethod
    {
        public static readonly BillingMethod Post = new BillingMethod("per post");
        public static readonly BillingMethod Email = new BillingMethod("per e-mail");
        public static readonly BillingMethod Econnect = new BillingMethod("via eConnect");

        private BillingMethod(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returns the name, so string formatting shows the label.
        /// </summary>
        public override string ToString() => Name;
    }
}
