/*
 * Contract for an optional password setting, with checkbox state, enabled and optional flags, a
 * tooltip, and a password with its confirmation.
 */
namespace JalraLia.NET.Common.Interfaces {
    public interface IPasswordSetModel {
        bool IsSetPasswordOptional { get; }
        bool IsSetPasswordChecked { get; set; }
        bool IsSetPasswordEnabled { get; }
        string Password { get; set; }
        string PasswordConfirm { get; set; }
        string IsSetPasswordCheckBoxTooltip { get; }
    }
}
