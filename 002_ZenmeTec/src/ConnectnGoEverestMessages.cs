/// <summary>
/// Holds the no-benefits notice as constants, one class per display language.
/// </summary>
public static class ConnectnGoEnglish
{

    public const string MSG_NO_BENEFITS_AVAILABLE = "NO BENEFITS AVAILABLE";

}

public static class ConnectnGoFrancais
{
    public const string MSG_NO_BENEFITS_AVAILABLE = "AUCUN BÉNÉFICE DISPONIBLE";
}
