/*
 * Names material configurations, each listing the king and pieces of both sides, and the kinds of
 * bound a score can carry.
 */
namespace RensaLio
{
    public enum MaterialRecog
    {
        NONE = 0,
        KK, KQK, KRK, KBK, KNK, KPK,
        KQKQ, KQKR, KQKB, KQKN, KQKP,
        KRKR, KRKB, KRKN, KRKP,
        KBKB, KBKN, KBKP,
        KNKN, KNKP,
        KQQK, KQRK, KQBK, KQNK, KQPK,
        KRRK, KRBK, KRNK, KRPK,
        KBBK,
        KNNK,
        KBNK,
        KBPK,
        KNPK,
        KBPKB,
    }

    public enum Bound
    {
        Lower, Upper, Exact, Fail
    }
}
