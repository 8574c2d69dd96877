/*
 * Bodies of the service's Web API (RESTfulAPIServer on HttpListener) and of the monitor
 * messages sent over the WebSocket (TaskWebSocket). Request keys follow the API's own
 * camelCase type names (textEdit, transcribeResult, playFlag, ...).
 */
using Newtonsoft.Json;

namespace VRRS100.Json
{
	/// <summary>
	/// A request with a type and its data; Data stays a JSON token and is read by type.
	/// </summary>
	[JsonObject("")]
	public class JsonWebAPIRequestBody {
		[JsonProperty("type")]
		public string Type { set; get; }
		[JsonProperty("data")]
		public object Data { set; get; }
	}

	/// <summary>
	/// Every response: Error is 0 on success and the API's NG code otherwise; Data holds the
	/// result or the message.
	/// </summary>
	[JsonObject("")]
	public class JsonWebAPIResponceBody {
		public JsonWebAPIResponceBody(long error) {
			Error = error;
		}
		[JsonProperty("error")]
		public long Error { set; get; }
		[JsonProperty("data")]
		public object Data { set; get; }
	}

	[JsonObject("")]
	public class JsonWebAPISelectTable {
		[JsonProperty("column")]
		public string Column { set; get; }
		[JsonProperty("where")]
		public string Where { set; get; }
	}

	[JsonObject("")]
	public class JsonWebAPIUpdateUser {
		[JsonProperty("userId")]
		public string UserId { set; get; }
		[JsonProperty("newPassword")]
		public string NewPassword { set; get; }
	}

	/// <summary>
	/// Change of the recordings in Id: Type names the change (textEdit, transcribeResult,
	/// playFlag, callReason, memo, customerId, customerName, delete) and Value its new value.
	/// </summary>
	[JsonObject("")]
	public class JsonWebAPIUpdateIndex {
		[JsonProperty("type")]
		public string Type { set; get; }
		[JsonProperty("id")]
		public long[] Id { set; get; }
		[JsonProperty("value")]
		public object Value { set; get; }
	}

	/// <summary>
	/// Value of a textEdit: the lattice entry Id gets Words.
	/// </summary>
	[JsonObject("")]
	public class JsonWebAPITextEdit {
		[JsonProperty("id")]
		public long Id { set; get; }
		[JsonProperty("words")]
		public string Words { set; get; }
	}

	/// <summary>
	/// One row of t_Notification as the clients get it.
	/// </summary>
	[JsonObject("")]
	public class JsonWebAPINotificationData {
		[JsonProperty("id")]
		public long Id { set; get; }
		[JsonProperty("time")]
		public long Time { set; get; }
		[JsonProperty("type")]
		public long Type { set; get; }
		[JsonProperty("code")]
		public uint Code { set; get; }
		[JsonProperty("data")]
		public string Data { set; get; }
	}

	[JsonObject("")]
	public class JsonWebAPIVersionInfo {
		[JsonProperty("data")]
		public JsonWebAPIVersionItem[] Data { set; get; }
	}
	[JsonObject("")]
	public class JsonWebAPIVersionItem {
		[JsonProperty("name")]
		public string Name { set; get; }
		[JsonProperty("version")]
		public string Version { set; get; }
	}

	[JsonObject("")]
	public class JsonWebAPIRubyDictationModel {
		[JsonProperty("model")]
		public string Model { set; get; }
		[JsonProperty("displayName")]
		public string DisplayName { set; get; }
		[JsonProperty("modelBase")]
		public string ModelBase { set; get; }
	}

	/// <summary>
	/// Monitor message over the WebSocket: the kind (notification) and the number of shown
	/// notices.
	/// </summary>
	[JsonObject("")]
	public class WebSocketNotificationCount {
		[JsonProperty("type")]
		public string Type { set; get; }
		[JsonProperty("count")]
		public long Count { set; get; }
	}
}
