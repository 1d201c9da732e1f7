/*
 * Sizes the cells of a GridLayoutGroup so that they fill their RectTransform, with the rect's size
 * multiplied by the canvas scale factor and the gaps between cells taken off first. Start caches
 * both components and does the first sizing. OnRectTransformDimensionsChange repeats the same
 * computation whenever the rect is resized. Which counts are positive picks the mode: both fixes
 * columns and rows, columns only derives height from width divided by ration, and rows only makes
 * square cells from the height. If neither count is positive, cell size is left unchanged, but
 * spacing is still set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoGridLayout : MonoBehaviour {

	/// <summary>
	/// Stays null until Start runs, so the resize callback does nothing before then.
	/// </summary>
	private GridLayoutGroup gridLayoutGroup;
	private RectTransform rect;
	public Canvas cv;

	public int paddingX;
	public int paddingY;

	public int collumnCount;
	public int rowCount;
	/// <summary>
	/// Width-to-height divisor, used only in the columns-only branch.
	/// </summary>
	public float ration = 2.5f;

	void Start () {

		gridLayoutGroup = GetComponent<GridLayoutGroup> ();
		rect = GetComponent<RectTransform> ();

		if (gridLayoutGroup != null && rect != null) {

			if (rowCount > 0 && collumnCount > 0) {

				// Example: width 1000, scaleFactor 1, 4 columns, paddingX 10 gives (1000 - 10*3)/4 =
				// 242.5. In columns-only mode the height is 242.5/2.5 = 97.
				gridLayoutGroup.cellSize = new Vector2 ((rect.rect.width*cv.scaleFactor - paddingX * (collumnCount-1))/collumnCount, (rect.rect.height*cv.scaleFactor - paddingY * (rowCount-1))/rowCount);

			} else if (rowCount <= 0 && collumnCount > 0) {

				gridLayoutGroup.cellSize = new Vector2 ((rect.rect.width*cv.scaleFactor - paddingX * (collumnCount-1))/collumnCount, ((rect.rect.width*cv.scaleFactor - paddingX * (collumnCount-1))/collumnCount)/ration);

			} else if (rowCount > 0 && collumnCount <= 0) {

				// Both sides come from the height, so the cells are square.
				gridLayoutGroup.cellSize = new Vector2 ((rect.rect.height*cv.scaleFactor - paddingY * (rowCount-1))/rowCount, (rect.rect.height*cv.scaleFactor - paddingY * (rowCount-1))/rowCount);

			}

			// The spacing equals the padding subtracted above, so cells plus gaps span the scaled
			// rect exactly.
			gridLayoutGroup.spacing = new Vector2 (paddingX, paddingY);
			
		}
		
	}

	/// <summary>
	/// The null check skips resizing until Start has cached both components.
	/// </summary>
	void OnRectTransformDimensionsChange(){

		if (gridLayoutGroup != null && rect != null) {

			if (rowCount > 0 && collumnCount > 0) {

				gridLayoutGroup.cellSize = new Vector2 ((rect.rect.width*cv.scaleFactor - paddingX * (collumnCount-1))/collumnCount, (rect.rect.height*cv.scaleFactor - paddingY * (rowCount-1))/rowCount);

			} else if (rowCount <= 0 && collumnCount > 0) {

				gridLayoutGroup.cellSize = new Vector2 ((rect.rect.width*cv.scaleFactor - paddingX * (collumnCount-1))/collumnCount, ((rect.rect.width*cv.scaleFactor - paddingX * (collumnCount-1))/collumnCount)/ration);

			} else if (rowCount > 0 && collumnCount <= 0) {

				gridLayoutGroup.cellSize = new Vector2 ((rect.rect.height*cv.scaleFactor - paddingY * (rowCount-1))/rowCount, (rect.rect.height*cv.scaleFactor - paddingY * (rowCount-1))/rowCount);

			}

			gridLayoutGroup.spacing = new Vector2 (paddingX, paddingY);
		}
	}
}
