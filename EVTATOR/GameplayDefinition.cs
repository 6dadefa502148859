/*
 * Base asset type for gameplay definitions: TryValidate rejects a blank stable ID and otherwise
 * defers to an overridable per-type check.
 */
using UnityEngine;

namespace EVTATOR
{
    public abstract class GameplayDefinition : ScriptableObject
    {
        [Tooltip("Стабильный уникальный идентификатор определения, используемый ECS и сохранёнными ссылками; не меняйте после выпуска контента без миграции.")]
        [SerializeField] private string stableId;

        public string StableId => stableId;

        public bool TryValidate(out string error)
        {
            if (string.IsNullOrWhiteSpace(stableId))
            {
                error = name + " requires a stable ID.";
                return false;
            }

            return TryValidateDefinition(out error);
        }

        /// <summary>
        /// The default accepts with a null error; subclasses override it, and it runs only after
        /// the stable ID check passes.
        /// </summary>
        protected virtual bool TryValidateDefinition(out string error)
        {
            error = null;
            return true;
        }
    }
}
