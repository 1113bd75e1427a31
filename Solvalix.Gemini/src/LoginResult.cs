/*
 * Possible login outcomes; Unknown is 0, so default(LoginResult) reads as Unknown.
 */
namespace Solvalix.Gemini
{
    public enum LoginResult
    {
        Unknown, Success, UserNotFound, PasswordMismatch, HasOpenId, RequiresProfile, RequiresProfileMatched, UserInactive, EmailExists, ForceNewPassword, AccountLocked, Require2FA
    }
}
