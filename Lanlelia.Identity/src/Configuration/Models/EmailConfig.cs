namespace Lanlelia.Configuration.Services.ConfigService.Models
{
    public class EmailConfig
    {
        public string From { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SmtpServer { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// The Bidding services' own mail account, read from its own settings section.
    /// </summary>
    public class BiddingEmailConfig : EmailConfig
    {
    }
}
