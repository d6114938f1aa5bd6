/*
 * Merges a list of user groups and a list of users into one object array for a multi-binding,
 * groups first: 2 groups and 3 users give 5 items, with the groups at 0–1 and the users at 2–4. A
 * single value is returned cast to an object array; any other count gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using GARVATRO.Database;

namespace FenvaRio
{
    public class GroupChildren : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object[] ret = null;

            if (values.Length == 2)
            {
                // values[0] must be List<UserGroup> and values[1] List<User>, otherwise the casts
                // throw.
                List<User> users = (List<User>)values[1];
                List<UserGroup> userGroups = (List<UserGroup>)values[0];
                ret = new object[users.Count + userGroups.Count];

                int i = 0;
                foreach (UserGroup ug in userGroups)
                {
                    ret[i] = ug;
                    i++;
                }

                foreach (User user in users)
                {
                    ret[i] = user;
                    i++;
                }
            }
            else if (values.Length == 1)
            {
                ret = (object[])values[0];
            }

            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
