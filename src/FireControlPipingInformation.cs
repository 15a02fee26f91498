/// <summary>
/// 喷淋的主子线信息
/// </summary>
public class FireControlPipingInformation
{
    /// <summary>
    /// The constructor sets nothing, so all three ids stay null until the caller assigns them.
    /// </summary>
    public FireControlPipingInformation()
    {
    }

    /// <summary>
    /// 主子线所在的楼层Id
    /// </summary>
    public string levelId { get; set; }

    /// <summary>
    /// 主/子线 PipeId
    /// </summary>
    public string pipeId { get; set; }

    /// <summary>
    /// 喷头 FamilyInstanceId
    /// </summary>
    public string familyInstanceId { get; set; }
}
