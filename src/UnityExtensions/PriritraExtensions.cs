/*
 * Extension helpers for lists and for localized label text. The list helpers make a shallow copy
 * and append only values not already present. The label helpers load text from the SqlText service
 * by key, format it when arguments are given, and then size the label. The GameObject overloads
 * apply the same call to every UILabel found by GetComponentsInChildren, which includes the object
 * itself, and every overload returns early on a null label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvbeDor;

namespace UnityExtensions
{
    public static class PriritraExtensions
    {
        /// <summary>
        /// This makes a new list holding the same elements, so reference-type items are shared with
        /// the source. A null list throws when enumerated.
        /// </summary>
        public static List<T> Clone<T>(this List<T> list)
        {
            List<T> copy = new List<T>();
            foreach (T item in list)
            {
                copy.Add(item);
            }
            return copy;
        }

        /// <summary>
        /// Each value is checked against the list as it grows, so duplicates inside input are added
        /// once. Duplicates already in list stay. Each Contains is a linear scan.
        /// </summary>
        public static void AddRangeUnique<T>(this List<T> list, List<T> input)
        {
            foreach (T value in input)
            {
                if (!list.Contains(value))
                {
                    list.Add(value);
                }
            }
        }

        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        public static void ReleaseAttachedSqlText(this GameObject gameObj)
        {
        }

        public static void SetLocalizedSqlTextBestFit(this UILabel label, string labelKey, float maxHeight = 0f, params object[] param)
        {
            if (label == null)
            {
                return;
            }
            // A null or empty param uses the loaded text as is, so a template with placeholders is
            // left unformatted rather than making string.Format throw.
            if (param == null || param.Count<object>() == 0)
            {
                label.text = Service.Get<SqlText>().LoadSqlText(labelKey, label.gameObject);
            }
            else
            {
                label.text = string.Format(Service.Get<SqlText>().LoadSqlText(labelKey, label.gameObject), param);
            }
            // The best-fit sizing runs after the text is set, so it measures the new text with the
            // maxHeight given (0 by default).
            GeneralExtensions.BestFitSize(label, maxHeight);
        }

        public static void SetLocalizedSqlTextBestFit(this GameObject label, string labelKey, float maxHeight = 0f, params object[] param)
        {
            if (label == null)
            {
                return;
            }
            UILabel[] componentsInChildren = label.GetComponentsInChildren<UILabel>();
            if (componentsInChildren != null)
            {
                foreach (UILabel childLabel in componentsInChildren)
                {
                    childLabel.SetLocalizedSqlTextBestFit(labelKey, maxHeight, param);
                }
            }
        }

        public static void SetLocalizedSqlText(this UILabel label, string labelKey, bool autoConstraint = true, params object[] param)
        {
            if (label == null)
            {
                return;
            }
            if (param == null || param.Count<object>() == 0)
            {
                label.text = Service.Get<SqlText>().LoadSqlText(labelKey, label.gameObject);
            }
            else
            {
                label.text = string.Format(Service.Get<SqlText>().LoadSqlText(labelKey, label.gameObject), param);
            }
            if (autoConstraint)
            {
                // Size constraining happens only when autoConstraint is true.
                GeneralExtensions.ConstraintSize(label);
            }
        }

        public static void SetLocalizedSqlText(this UILabel label, Unit unit, bool autoConstraint = true)
        {
            if (label == null || unit == null || unit.getMetaUnitData() == null)
            {
                return;
            }
            // The key comes from the UNIT_NAME_TEXT format and the unit's meta ID. An empty
            // argument array is passed so the loaded text is used unformatted.
            label.SetLocalizedSqlText(string.Format(LocalizationConstant.UNIT_NAME_TEXT, unit.getMetaUnitData().ID), autoConstraint, new object[0]);
        }

        public static void SetLocalizedSqlText(this UILabel label, uint unitID, bool autoConstraint = true)
        {
            if (label == null)
            {
                return;
            }
            // This builds the same unit-name key as the Unit overload, but from a raw ID with no
            // check that the ID exists.
            label.SetLocalizedSqlText(string.Format(LocalizationConstant.UNIT_NAME_TEXT, unitID), autoConstraint, new object[0]);
        }

        public static void SetLocalizedSqlText(this GameObject label, string labelKey, bool autoConstraint = true, params object[] param)
        {
            if (label == null)
            {
                return;
            }
            UILabel[] componentsInChildren = label.GetComponentsInChildren<UILabel>();
            if (componentsInChildren != null)
            {
                foreach (UILabel childLabel in componentsInChildren)
                {
                    childLabel.SetLocalizedSqlText(labelKey, autoConstraint, param);
                }
            }
        }

        public static void SetLocalizedSqlText(this GameObject label, Unit unit, bool autoConstraint = true, params object[] param)
        {
            if (label == null || unit == null || unit.getMetaUnitData() == null)
            {
                return;
            }
            UILabel[] componentsInChildren = label.GetComponentsInChildren<UILabel>();
            // This builds the key from the literal "UNITNAME_{0}" pattern rather than
            // LocalizationConstant.UNIT_NAME_TEXT. Any param values are passed on to each child
            // label.
            string labelKey = string.Format("UNITNAME_{0}", unit.getMetaUnitData().ID.ToString());
            if (componentsInChildren != null)
            {
                foreach (UILabel childLabel in componentsInChildren)
                {
                    childLabel.SetLocalizedSqlText(labelKey, autoConstraint, param);
                }
            }
        }

        /// <summary>
        /// A static wrapper around the SqlText service lookup, for callers with no label to set.
        /// </summary>
        public static string LoadSqlText(string labelKey, GameObject refObj)
        {
            return Service.Get<SqlText>().LoadSqlText(labelKey, refObj);
        }
    }
}
