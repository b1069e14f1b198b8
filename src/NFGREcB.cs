/// <summary>
/// The optional store service that the shop (fWQaNPB) and its items (ShopItem) may be given. The
/// kept code only keeps a reference to it and calls none of its members; nothing binds one in this
/// build, so both get null (the parameter is optional).
/// </summary>
public interface NFGREcB
{
}
