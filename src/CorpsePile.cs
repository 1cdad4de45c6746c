/*
 * Hides the obstacle's renderer GameObject at once, then shows it again after the given delay in
 * seconds, using a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	public class CorpsePile : MapObstacleComponent
	{
		public void ConfigureCorpse(float visualDelay)
		{
			StartCoroutine(this.ProcessShowAfterDelay(visualDelay));
		}

		private IEnumerator ProcessShowAfterDelay(float delay)
		{
			_mapObstacle.Renderer.gameObject.SetActive(false);

			yield return new WaitForSeconds(delay);

			_mapObstacle.Renderer.gameObject.SetActive(true);
		}
	}
}
