namespace logSystem.Model
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public class modelUsers
    {
    }
}
