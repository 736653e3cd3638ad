namespace LedgerClient;

/// <summary>
/// Calm, tester-facing strings.
/// </summary>
public static class Brand
{
    public const string ProductName = "CallaNo";
    public const string Version = "0.1.0";
    public const string FixtureUrl = "https://fixture.example/ledger-fixture/";
    public const string FixtureHost = "fixture.example";

    public const string AboutText =
        "CallaNo 0.1.0\n\n" +
        "Tester build - fixture instance, sample custody data only; the production custody service is not reachable from this build.\n\n" +
        "(c) PelraNor Technologies LLC - Proprietary - Company Intellectual Property";

    public const string UnreachableText =
        "The fixture Ledger service could not be reached. Check the network connection, then choose Retry. " +
        "This tester build opens only the fixture instance (sample custody data); the production custody service is not reachable from this build.";

    public const string StartupFailureText =
        "CallaNo could not start its display surface. " +
        "Please reinstall the tester build; if the problem continues, report it with this message.";

    public const string UnexpectedFaultText =
        "CallaNo hit an unexpected problem and cannot continue. No custody data was changed by this build.";

    public const string Bg = "#0d1b2a";
    public const string Text = "#fefefe";
}
