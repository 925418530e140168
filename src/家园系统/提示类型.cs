namespace 家园系统
{
    /// <summary>
    /// 家园提示 的消息种类，决定提示底色。
    /// </summary>
    public enum 提示类型
    {
        信息,
        成功,
        失败
    }
}
