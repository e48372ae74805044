/*
 * Account credentials and login sent with each upload request.
 */
namespace PrinterMonitor.Storage
{
    [System.Serializable()]
    public class UserAccount
    {

        public string email { get; set; }

        public string passhash { get; set; }

        public string account_login { get; set; }

    }
}
