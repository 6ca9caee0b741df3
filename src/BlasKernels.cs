internal static class BlasKernels
{
}
