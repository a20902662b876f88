/*
 * Supplies the client's look and texts as a plain object of public fields. The constructor fills
 * every color, label, link and flag with a built-in default set, so a new instance is complete
 * without further setup. Nested setup classes group the settings for the logo, the general text,
 * the portal link, the prepaid password reset and each button. The outer class holds one instance
 * per area, and callers read or overwrite the fields directly; nothing validates them.
 */
using System.Windows.Media;

namespace Client.Entities {
  public class Branding {
    public int Version;
    public string Id;
    public string Title;

    public class LogoSetup {
      public bool Use;
      public bool Background;
      public Color BackgroundColor;
      public string Filename;
      public int Margin;
    }
    public class TextSetup {
      public Color ForgroundColor;
      public bool Bold;
      public bool ShowFeatureText;
      public bool HidePriceText;
    }
    public class PortalSetup {
      public string Text;
      public bool Bold;
      public Color Color;
      public Color BorderColor;
      public Color TextColor;
      public string Url;
    }
    public class PrepaidSetup {
      public string PasswordResetUrl;
    }
    /// <summary>
    /// A single shape serves all six buttons, but each button field below gets its own instance, so
    /// changing one button never affects another.
    /// </summary>
    public class ButtonSetup {
      public string Text;
      public bool Bold;
      public Color Color;
      public Color BorderColor;
      public Color TextColor;
    }
    public Color BackgroundColor;

    public LogoSetup Logo;
    public TextSetup Text;
    public PortalSetup Portal;
    public PrepaidSetup Prepaid;
    public ButtonSetup ButtonSend;
    public ButtonSetup ButtonSendFax;
    public ButtonSetup ButtonPostalOutBox;
    public ButtonSetup ButtonUpdate;
    public ButtonSetup ButtonSettings;
    public ButtonSetup ButtonLogin;

    public Branding() {
      // The built-in set starts at Version 0 with the Id "Default"; this class itself never
      // compares either value.
      Version = 0;
      Id = "Default";
      Title = "lorbeVel digiBrief Client";
      // Every default sets alpha to 255 explicitly because a default-constructed WPF Color has all
      // channels at zero and would be fully transparent.
      BackgroundColor = new Color() {R = 226, G = 226, B = 229, A = 255};
      // The logo is off by default, with no file name and no margin, and its background color
      // equals the window background (226, 226, 229).
      Logo = new LogoSetup() {
        Use = false,
        Background = false,
        BackgroundColor = new Color() {R = 226, G = 226, B = 229, A = 255},
        Filename = null,
        Margin = 0
      };
      // Default text is black and not bold, with the feature text not shown and the price text not
      // hidden.
      Text = new TextSetup {
        ForgroundColor = new Color() {R = 0, G = 0, B = 0, A = 255},
        Bold = false,
        ShowFeatureText = false,
        HidePriceText = false
      };
      Portal = new PortalSetup {
        Text = "Web-Portal / Hilfe",
        Bold = false,
        Color = new Color() {R = 221, G = 221, B = 221, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255},
        Url = "https://portal.example/login/"
      };
      Prepaid = new PrepaidSetup() {
        PasswordResetUrl = "https://portal.example/lost-password/"
      };
      // Both send buttons default to the same green (60, 179, 113). The other four buttons use the
      // light grey (221, 221, 221) that the portal link also uses, and all of them have a grey
      // border (112) and black text.
      ButtonSend = new ButtonSetup {
        Text = "per digiBrief versenden",
        Bold = false,
        Color = new Color() {R = 60, G = 179, B = 113, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255}
      };
      ButtonSendFax = new ButtonSetup {
        Text = "per FAX versenden",
        Bold = false,
        Color = new Color() {R = 60, G = 179, B = 113, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255}
      };
      ButtonPostalOutBox = new ButtonSetup {
        Text = "Postausgangsbuch",
        Bold = false,
        Color = new Color() {R = 221, G = 221, B = 221, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255}
      };
      ButtonUpdate = new ButtonSetup {
        Text = "Jetzt updaten?",
        Bold = false,
        Color = new Color() {R = 221, G = 221, B = 221, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255}
      };
      ButtonSettings = new ButtonSetup {
        Text = "Einstellungen",
        Bold = false,
        Color = new Color() {R = 221, G = 221, B = 221, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255}
      };
      ButtonLogin = new ButtonSetup {
        Text = "Anmelden",
        Bold = false,
        Color = new Color() {R = 221, G = 221, B = 221, A = 255},
        BorderColor = new Color() {R = 112, G = 112, B = 112, A = 255},
        TextColor = new Color() {R = 0, G = 0, B = 0, A = 255}
      };
    }
  }
}
