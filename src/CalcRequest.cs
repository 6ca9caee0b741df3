internal enum CalcRequest
{
}
