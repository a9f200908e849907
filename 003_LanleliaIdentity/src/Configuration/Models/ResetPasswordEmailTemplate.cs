namespace Lanlelia.Configuration.Services.ConfigService.Models
{
    /// <summary>
    /// Content holds the placeholders {FullName} and {Link}.
    /// </summary>
    public class ResetPasswordEmailTemplate
    {
        public string Content { get; set; }
    }

    public class BiddingResetPasswordEmailTemplate : ResetPasswordEmailTemplate
    {
        public string Subject { get; set; }
    }
}
