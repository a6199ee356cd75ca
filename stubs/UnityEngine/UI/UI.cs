// Stand-in for Unity's UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems): state holders only.
namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = string.Empty;
	}

	public class Image : Graphic { }

	public class RawImage : Graphic {
		public Texture texture;
	}

	public class Selectable : Behaviour {
		public bool interactable = true;
	}

	public class Button : Selectable { }

	public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }

	public interface IPointerDownHandler : IEventSystemHandler {
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler {
		void OnPointerUp(PointerEventData eventData);
	}

	public class EventSystem : MonoBehaviour { }

	public class BaseEventData {
		/// <summary>
		/// The event system argument is ignored here; Unity's BaseEventData keeps it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
