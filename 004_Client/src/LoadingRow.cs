/*
 * Holds a single message text for one row.
 */
namespace Client
{
    public class LoadingRow
    {
        public string Message { get; set; }
    }
}
