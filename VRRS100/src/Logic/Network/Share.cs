/*
 * Connects to a network share through the Win32 calls in NativeMethods, queries its free space,
 * and keeps the server path and credentials only while a connection has succeeded. Connect first
 * drops any earlier connection. DisConnect always clears the stored fields. GetDiskFreeSpace uses
 * the stored path, so it works only after a successful Connect.
 */
using System;

namespace VRRS100.Logic.Network
{
    public class Share
    {
        /// <summary>
        /// Return codes from WNetAddConnection2 that Connect treats as success.
        /// </summary>
        public enum TypeShareErrorCode : int
        {
            NoError = 0,
            ErrorSessionCredentialConflict = 1219,
        }

		/// <summary>
		/// Non-null only after a successful Connect, and Connected tests only this field.
		/// </summary>
		private string _server;
		private string _user;
		private string _password;

		//public

		public bool Connected { get { return (_server == null) ? (false):(true); } }


		public Share()
		{
			_server = null;
			_user = null;
			_password = null;
		}

		/// <summary>
		/// Returns true only when the share was added; on every failure path, including an
		/// exception, all three fields end up null.
		/// </summary>
		public bool Connect(string server, string user, string password)
		{
			try
			{
				//接続中
				if(_server != null)
				{
					//ネットワークドライブ切断
					this.DisConnect();
				}

				//ネットワークドライブ接続
				if(server != null && server.Length > 0)
				{
					NativeMethods.NETRESOURCE netRes = new NativeMethods.NETRESOURCE();

					netRes.dwScope = 0;
					netRes.dwType = 1;
					netRes.dwDisplayType = 0;
					netRes.dwUsage = 0;
					netRes.lpLocalName = "";
					netRes.lpRemoteName = server;		//サーバ名指定 \\サーバ名\共有名
					netRes.lpProvider = "";

					// 切断(接続が残っている場合があるので)
					int res = NativeMethods.WNetCancelConnection2(server, 0, true);

					//接続
					res = NativeMethods.WNetAddConnection2(ref netRes, password, user, 0);
					// ErrorSessionCredentialConflict is accepted like zero, so an existing session
					// to the server counts as connected and the new credentials are stored.
					if((res == 0)||(res == (int)TypeShareErrorCode.ErrorSessionCredentialConflict))
					{
						_server = server;
						_user = user;
						_password = password;

						//ネットワークドライブ接続成功
						Logic.Sys.Log.WriteLog(string.Format("ネットワークドライブ接続。{0}", server), Logic.Sys.Log.TypeNLog.Info);
					}
					else
					{
						//ネットワークドライブ接続失敗
						Logic.Sys.Log.WriteLog(string.Format("ネットワークドライブ接続失敗。{0}", server), Logic.Sys.Log.TypeNLog.Warn);
						_server = null;
						_user = null;
						_password = null;
					}
				}
				else
				{
					//ネットワークドライブ接続失敗
					Logic.Sys.Log.WriteLog("ネットワークドライブ接続失敗。接続先未指定", Logic.Sys.Log.TypeNLog.Warn);
					_server = null;
					_user = null;
					_password = null;
				}
			}
			catch (Exception ex)
			{
				//ネットワークドライブ接続失敗
				Logic.Sys.Log.WriteLog(string.Format("ネットワークドライブ接続失敗。{0}", ex.Message), Logic.Sys.Log.TypeNLog.Warn);
				_server = null;
				_user = null;
				_password = null;
			}

			//接続結果返却
			if(_server == null)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The finally block clears the fields even when cancelling throws, so Connected is always
		/// false afterwards.
		/// </summary>
		public void DisConnect()
		{
			try
			{
				//ネットワークドライブ切断
				int res = NativeMethods.WNetCancelConnection2(_server, 0, true);

				Logic.Sys.Log.WriteLog(string.Format("ネットワークドライブ切断。{0}", _server), Logic.Sys.Log.TypeNLog.Info);
			}
			catch (Exception ex)
			{
				//ネットワークドライブ切断失敗
				Logic.Sys.Log.WriteLog(string.Format("ネットワークドライブ切断失敗。{0}", ex.Message), Logic.Sys.Log.TypeNLog.Warn);
			}
			finally
			{
				_server = null;
				_user = null;
				_password = null;
			}
		}

		public bool GetDiskFreeSpace(out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
		{
			// Zeroed first so every false return leaves all three values at 0.
			freeBytesAvailable = 0;
			totalNumberOfBytes = 0;
			totalNumberOfFreeBytes = 0;

			try
			{
				if(_server != null && _server.Length > 0)
				{
					//容量取得
					bool res = NativeMethods.GetDiskFreeSpaceEx(_server, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
					if(res == false)
					{
						//アクセス不可
						Logic.Sys.Log.WriteLog("ネットワークドライブ容量取得失敗。", Logic.Sys.Log.TypeNLog.Warn);
					}
					return res;
				}
				else
				{
					//ドライブ未指定
					Logic.Sys.Log.WriteLog("ネットワークドライブ容量取得失敗。ドライブ未指定", Logic.Sys.Log.TypeNLog.Warn);
					return false;
				}
			}
			catch (Exception ex)
			{
				//ネットワークドライブ容量取得失敗
				Logic.Sys.Log.WriteLog(string.Format("ネットワークドライブ容量取得失敗。{0}", ex.Message), Logic.Sys.Log.TypeNLog.Warn);
				return false;
			}
		}

		/// <summary>
		/// Uses string equality, so null and empty differ. For example, after a failed
		/// Connect(@"\\srv\share", "u", "p") the fields are null, so the same three values return
		/// true here and a caller can retry.
		/// </summary>
		public bool CheckSettingChange(string server, string user, string password)
		{
			if((server != _server)||(user != _user)||(password != _password))
			{
				//設定変更
				return true;
			}
			else
			{
				//設定変わらず
				return false;
			}
		}
    }
}
