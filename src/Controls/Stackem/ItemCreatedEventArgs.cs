namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Arguments passed for a new item being created in GenericItemStackemPage
    /// </summary>
    public class ItemCreatedEventArgs
    {
        /// <summary>
        /// The item being created
        /// </summary>
        public object Item { get; set; }
    }
}
