/***
 * Individual forum item object
 ***/
public class InboxForumItem
{
	/// <summary>
	/// Forum item fields are filled only through Load, since their setters are private.
	/// </summary>
	public InboxForumItem()
	{
	}

	public string Title {
		get ; private set ;
	}

	public string Byline {
		get ; private set ;
	}

	public string Image {
		get ; private set ;
	}

	public string TargetUri {
		get ; private set ;
	}

	/// <summary>
	/// On JSON null this returns early and leaves the four properties as they were. Otherwise each
	/// property is overwritten from its key, and the "uri" key fills TargetUri.
	/// </summary>
	public void Load(Json.Value json) {
		if (json.IsNull) {
			return;
		}
		this.Title = json["title"].AsString;
		this.Byline = json["byline"].AsString;
		this.Image = json["image"].AsString;
		this.TargetUri = json["uri"].AsString;
	}
	
	/// <summary>
	/// Parse returns null for JSON null instead of an empty item.
	/// </summary>
	public static InboxForumItem Parse(Json.Value json) {
		if (json.IsNull) {
			return null;
		}
		InboxForumItem ret = new InboxForumItem();
		ret.Load(json);
		return ret;
	}
}
