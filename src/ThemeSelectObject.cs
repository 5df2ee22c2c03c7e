/*
 * Holds one value per theme and picks the one for the active theme. Each nested selector has one
 * field per theme. The result property looks up the theme at ThemeInfo.currentIndex in a
 * fixed-order array. Subclasses expose the bool, string and GameObject-array selectors as
 * inspector fields. The index order comes from the objects array, not from the order of the field
 * declarations.
 */
using UnityEngine;

public class ThemeSelectObject : MonoBehaviour
{
    [System.Serializable]
    public class ThemeSelectGameObjectArray : ThemeObjectSelector<GameObject[]>
    {
    }
    [System.Serializable]
    public class ThemeSelectBool : ThemeObjectSelector<bool>
    {
    }

    [System.Serializable]
    public class ThemeSelectString : ThemeObjectSelector<string>
    {
    }

    public class ThemeObjectSelector<T>
    {
        [Header("Brakes")]
        public T dustyCanyon;
        public T magicFields;
        public T apocalypseDown;
        public T spookyFields;
        public T chinaTheme;
        public T japanTheme;
        public T noirTheme;

        [Header("Rider")]
        public T nevada;
        public T sinCityTheme;

        [Header("Common")]
        public T failyFields;
        public T frostySteeps;
        public T xmas;

        /// <summary>
        /// Built once on first access, so later changes to the theme fields are not picked up by
        /// result.
        /// </summary>
        private T[] _objects;
        protected T[] objects
        {
            get
            {
                if (_objects == null)
                {
                    // Index order is 0 failyFields, 1 dustyCanyon, 2 frostySteeps, 3 magicFields
                    // and so on up to 9 noirTheme, so currentIndex 3 yields magicFields. nevada
                    // and sinCityTheme are not in the array, so no index selects them.
                    _objects = new T[]
                    {
                        failyFields,
                        dustyCanyon,
                        frostySteeps,
                        magicFields,
                        apocalypseDown,
                        spookyFields,
                        xmas,
                        chinaTheme,
                        japanTheme,
                        noirTheme,
                    };
                }
                return _objects;
            }
        }

        public virtual T result {
            get {
                // An index outside 0 to 9 throws IndexOutOfRangeException.
                return objects[ThemeInfo.currentIndex];
            }
        }
    }
}
