// Stand-in for UniRx.CombineLatestFunc<T1, T2, T3, T4, T5, TR>: the selector of a 5-source CombineLatest.
namespace UniRx
{
    public delegate TR CombineLatestFunc<in T1, in T2, in T3, in T4, in T5, out TR>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
}
