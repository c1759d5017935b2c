/*
 * Result codes of an extraction check, split into other errors and password errors.
 */
namespace RaldaLor.Utils
{
    public enum ExtractCheckResult
    {
        Ok,
        OtherError1,
        OtherError2,
        PasswordError1_1,
        PasswordError1_2,
        PasswordError2
    }
}
