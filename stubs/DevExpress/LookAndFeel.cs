// Stand-in for DevExpress (DevExpress.LookAndFeel): skins are not drawn, the chosen skin name is only recorded.
namespace DevExpress.LookAndFeel
{
	/// <summary>A named skin.</summary>
	public class SkinStyle
	{
		public static readonly SkinStyle Office2019Colorful = new SkinStyle("Office 2019 Colorful");

		public SkinStyle(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The application's look and feel: records the active skin name.</summary>
	public class UserLookAndFeel
	{
		public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

		public string ActiveSkinName { get; private set; }

		public void SetSkinStyle(string skinName)
		{
			ActiveSkinName = skinName;
		}

		public void SetSkinStyle(SkinStyle skinStyle)
		{
			ActiveSkinName = skinStyle.Name;
		}
	}
}
