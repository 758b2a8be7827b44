/// <summary>
/// The system config the hall's dialogs read (rule page, update notice); NetManager loads it from
/// the "systemconfig" part of StreamingAssets/settings.json.
/// </summary>
public class SystemConfigData
{
	public string ruleintroduceurl = string.Empty;
	public UpdateInfo updateInfo = new UpdateInfo();

	public class UpdateInfo
	{
		public string downloadurl = string.Empty;
		//1: 强制更新
		public int ismust;
		public string updateinfo = string.Empty;
	}
}
