namespace ZenmeTec.AnyCard.Client
{
}
