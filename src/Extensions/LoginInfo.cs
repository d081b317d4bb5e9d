// Stand-in for the product's sign-in service, which is not rebuilt here: LoginInfo holds the
// signed-in user and company that its caller (the sign-in page, a test, the example) sets. It signs
// nobody in by itself.
namespace BrateRex.Qx.Extensions
{
    public static class LoginInfo
    {
        public static string UserId { get; set; }
        public static string CompanyCode { get; set; }
    }
}
