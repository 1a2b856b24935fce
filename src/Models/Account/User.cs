/*
 * Stores a user account row in SQLite and checks passwords against a salted PBKDF2 hash.
 * SetPassword draws a fresh random salt, derives a hash from the password joined with WorkerUID,
 * and stores the Base64 hash with the salt. IsPassword repeats that derivation with the stored
 * salt and compares the strings, so WorkerUID must be set before SetPassword and stay unchanged
 * afterward.
 */
using Newtonsoft.Json;
using SQLite;
using System.Security.Cryptography;

namespace IxnoTo.EltaNix.Models.Account;

public class User
{
    private const int ITERATIONS = 10002;
    private const int SALT_BYTE_SIZE = 24;
    private const int HASH_BYTE_SIZE = 24;

    /// <summary>
    /// Id maps the SQLite primary key onto SyncID and is left out of JSON, while SyncID is ignored
    /// by SQLite, so the key is stored once, under Id.
    /// </summary>
    [JsonIgnore]
    [PrimaryKey]
    public Guid Id { get => this.SyncID; set => this.SyncID = value; }
    [Ignore]
    public Guid SyncID { get; set; }
    public int EnterpriseUID { get; set; }
    public int UserUID { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string DomainName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public byte[] PasswordSalt { get; set; }
    public string ExternalID2 { get; set; }
    public string EnterpriseName { get; set; }
    public int WorkerUID { get; set; }
    public string Roles { get; set; }
    public string Disciplines { get; set; }

    public DateTime LastLoginDate { get; set; }
    public DateTime LastServerLoginDate { get; set; }
    public DateTime LastSyncTime { get; set; }
    public long LastSyncTimeUTC { get; set; }

    public string Token { get; set; }
    public int AcknowledgedSystemMessageID { get; set; }

    /// <summary>
    /// Boolean value that indicates whether biometric authentication is enabled or not.
    /// </summary>
    public bool EnableBiometricAuthentication { get; set; }

    public User() { }

    public void InitializeNew()
    {
    }

    public bool IsPassword(string password)
    {
        // With no salt stored, no password was ever set, so the check returns false.
        if (PasswordSalt != null && PasswordSalt.Length > 0)
        {
            if (!String.IsNullOrWhiteSpace(Password))
            {
                // The WorkerUID is appended to the password text, e.g. "abc" with WorkerUID 7
                // becomes "abc7", matching SetPassword.
                using (var pbkdf2 = new Rfc2898DeriveBytes($"{password}{this.WorkerUID}", PasswordSalt))
                {
                    pbkdf2.IterationCount = ITERATIONS;
                    // The 24 derived bytes encode to a 32-character Base64 string, the same form
                    // SetPassword stores.
                    return (Convert.ToBase64String(pbkdf2.GetBytes(HASH_BYTE_SIZE)) == this.Password);
                }
            }
        } else
        {
            return false;
        }

        return false;
    }

    public void SetPassword(string password)
    {
        // A new salt on each call means setting the same password twice stores different hashes.
        var salt = RandomNumberGenerator.GetBytes(SALT_BYTE_SIZE);

        using (var pbkdf2 = new Rfc2898DeriveBytes($"{password}{this.WorkerUID}", salt))
        {
            pbkdf2.IterationCount = ITERATIONS;
            this.Password = Convert.ToBase64String(pbkdf2.GetBytes(HASH_BYTE_SIZE));
            this.PasswordSalt = salt;
        }
    }
}
