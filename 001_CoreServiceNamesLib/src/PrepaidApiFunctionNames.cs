/*
 * Names the five functions of the prepaid API as constants and collects them in AllNames. The list
 * follows declaration order, which is not a call order.
 */
namespace CoreServiceNamesLib
{
    public class PrepaidApiFunctionNames
    {
        public const string CreateToken = "CreateToken";
        public const string GetUserId = "GetUserId";
        public const string GetBalance = "GetBalance";
        public const string GetTransactions = "GetTransactions";
        public const string DoTransaction = "DoTransaction";

        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            CreateToken,
            GetUserId,
            GetBalance,
            GetTransactions,
            DoTransaction
        };
    }
}
