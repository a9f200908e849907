namespace Lanlelia.Configuration.Services.ConfigService.Models
{
    /// <summary>
    /// Content holds the placeholders {FullName} and {Link}. BaseUrl is the site's own address
    /// that the link is made on, so it never takes the host of the request.
    /// </summary>
    public class ResetPasswordEmailTemplate
    {
        public string Content { get; set; }
        public string BaseUrl { get; set; }
    }

    public class BiddingResetPasswordEmailTemplate : ResetPasswordEmailTemplate
    {
        public string Subject { get; set; }
    }
}
