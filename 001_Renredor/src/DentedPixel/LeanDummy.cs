/*
 * Declares an empty class in the DentedPixel namespace, with no state or behavior.
 */
using UnityEngine;
namespace DentedPixel {
	public class LeanDummy {
      
	}
}
