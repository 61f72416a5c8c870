using System.Collections.Generic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// The user's data kept on the device in PlayerPrefs: the guest credentials, the server UID, the
/// item use not yet reported to the server and the tutorials already read.
/// </summary>
public class UserManager : TMonoSingleton<UserManager>
{
	/// <summary>
	/// The user's data as loaded from PlayerPrefs.
	/// </summary>
	public class UserPropertyData
	{
		public string userID;
		public string userPW;
		public string userUID;
		public List<int> ReadTutorialList = new List<int>();
	}

	private const string m_kUserIDKey = "UserID";
	private const string m_kUserPWKey = "UserPW";
	private const string m_kUserUIDKey = "UserUID";
	private const string m_kItemUseKey = "UserItemUse";
	private const string m_kReadTutorialKey = "UserReadTutorial";

	private UserPropertyData m_userProperty;

	/// <summary>
	/// Item use recorded since the last login or stage report; sent with the next login.
	/// </summary>
	private List<ItemInfo> m_itemUseList;

	public UserPropertyData UserProperty
	{
		get { return m_userProperty; }
	}

	public override void Initialize()
	{
		loadUserData();
	}

	public override void Destroy()
	{
	}

	/// <summary>
	/// Saves the device credentials, which the next login uses.
	/// </summary>
	public void SaveUserInfo(string id, string password)
	{
		m_userProperty.userID = id;
		m_userProperty.userPW = password;
		PlayerPrefs.SetString(m_kUserIDKey, id);
		PlayerPrefs.SetString(m_kUserPWKey, password);
		PlayerPrefs.Save();
	}

	public void SaveUserUID(string uid)
	{
		m_userProperty.userUID = uid;
		PlayerPrefs.SetString(m_kUserUIDKey, uid);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Records the items used so far (the whole list, replacing the one before), so the use
	/// reaches the server with the next login even when the game ends first.
	/// </summary>
	public void SetItemUse(List<ItemInfo> itemUseList)
	{
		m_itemUseList = new List<ItemInfo>();
		foreach (ItemInfo info in itemUseList)
		{
			m_itemUseList.Add(new ItemInfo { ItemID = info.ItemID, Count = info.Count });
		}
		saveItemUse();
	}

	public List<ItemInfo> GetItemUseList()
	{
		return m_itemUseList;
	}

	/// <summary>
	/// Called once the server has the item use (login, stage clear).
	/// </summary>
	public void ClearItemUseInfo()
	{
		m_itemUseList.Clear();
		saveItemUse();
	}

	public void AddReadTutorial(int tutorialKey)
	{
		if (m_userProperty.ReadTutorialList.Contains(tutorialKey))
		{
			return;
		}

		m_userProperty.ReadTutorialList.Add(tutorialKey);
		PlayerPrefs.SetString(m_kReadTutorialKey, string.Join(",", m_userProperty.ReadTutorialList));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Deletes the user's data from the device, so the next start joins as a new guest.
	/// </summary>
	public void ResetUserData()
	{
		PlayerPrefs.DeleteKey(m_kUserIDKey);
		PlayerPrefs.DeleteKey(m_kUserPWKey);
		PlayerPrefs.DeleteKey(m_kUserUIDKey);
		PlayerPrefs.DeleteKey(m_kItemUseKey);
		PlayerPrefs.DeleteKey(m_kReadTutorialKey);
		PlayerPrefs.Save();
		loadUserData();
	}

	private void loadUserData()
	{
		m_userProperty = new UserPropertyData();
		m_userProperty.userID = PlayerPrefs.GetString(m_kUserIDKey, string.Empty);
		m_userProperty.userPW = PlayerPrefs.GetString(m_kUserPWKey, string.Empty);
		m_userProperty.userUID = PlayerPrefs.GetString(m_kUserUIDKey, string.Empty);

		foreach (string key in PlayerPrefs.GetString(m_kReadTutorialKey, string.Empty).Split(','))
		{
			if (key.Length > 0)
			{
				m_userProperty.ReadTutorialList.Add(int.Parse(key));
			}
		}

		// Saved as "itemID:count" pairs separated by commas.
		m_itemUseList = new List<ItemInfo>();
		foreach (string pair in PlayerPrefs.GetString(m_kItemUseKey, string.Empty).Split(','))
		{
			if (pair.Length > 0)
			{
				string[] values = pair.Split(':');
				m_itemUseList.Add(new ItemInfo { ItemID = int.Parse(values[0]), Count = int.Parse(values[1]) });
			}
		}
	}

	private void saveItemUse()
	{
		List<string> pairs = new List<string>();
		foreach (ItemInfo info in m_itemUseList)
		{
			pairs.Add(info.ItemID + ":" + info.Count);
		}
		PlayerPrefs.SetString(m_kItemUseKey, string.Join(",", pairs));
		PlayerPrefs.Save();
	}
}
