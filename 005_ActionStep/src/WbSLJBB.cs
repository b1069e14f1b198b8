// Milestones of the free ad lessons that are reported once reached (Analytics.FVBZCRA): the first and
// the fourth ad of the first lesson. Obfuscated name with no plain declaration, written from its callers.
public enum WbSLJBB
{
    L1AD1,
    L1AD4
}
