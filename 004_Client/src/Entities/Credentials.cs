/*
 * Carries login data: a user name, two password forms and a save-option flag.
 */
namespace Client.Entities {
  public class Credentials {
    public string Username { get; set; }
    public string Password { get; set; }
    public string ClearPassword { get; set; }
    public bool SaveOptionValue { get; set; }
  }
}
