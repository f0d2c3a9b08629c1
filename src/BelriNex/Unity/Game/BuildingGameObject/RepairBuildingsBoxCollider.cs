/*
 * Logs the name of the nearest collider hit by a ray cast from the main camera through the
 * pointer-down position, or "No hit".
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public class RepairBuildingsBoxCollider : MonoBehaviour, IPointerDownHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			// Convert the mouse screen position to ray world position
			Ray ray = Camera.main.ScreenPointToRay(eventData.position);
			
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit))
			{
				Debug.Log(hit.collider.name, hit.collider.gameObject);
			}
			else
			{
				Debug.Log("No hit");
			}
		}
	}
}
