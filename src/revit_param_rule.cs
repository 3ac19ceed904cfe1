/*
 * Holds rules loaded from a CSV that say, for each parameter name, which Revit parameter group a
 * family parameter goes into and whether it is a type or an instance parameter. Lookups scan the
 * rule list in order, match names ignoring case, and turn the stored text into a group or a type
 * flag.
 */
namespace ixdetro
{
    using Telvotro_Lib;

    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    /*
     * take a building MEL.csv with header [attribute,datatype,category] and create a custom parameter rule set.
     * query a parameter for telvotro csv name parameter rule csv name is used.
     * 
     * */

    public class Param_Rule_Record
    {
        public string parameter_name { get; set; }
        public string parameter_type { get; set; }
        public string parameter_category { get; set; }

        // default values  : parameter_type = "Instance" , parameter_category = "Data"
    }

    public class Param_Rule_Result
    {
       /// <summary>
       /// Filled only by try_parse_param_rules; until then every lookup finds nothing.
       /// </summary>
       private List<Param_Rule_Record> rules = new List<Param_Rule_Record>();

       
        private string get_param_type_str( string param_name )
        {
            // The first match wins, so a duplicate name later in the CSV is ignored; no match
            // returns an empty string.
            foreach( var x in rules)
            {
                if ( x.parameter_name.Equals(param_name, StringComparison.CurrentCultureIgnoreCase)) // ignore case
                {
                    return x.parameter_type;
                }

            }
            return "";
        }

        private string get_param_category_str(string param_name)
        {
            foreach (var x in rules)
            {
                if (x.parameter_name.Equals(param_name, StringComparison.CurrentCultureIgnoreCase)) // ignore case
                {
                    return x.parameter_category;
                }

            }
            return "";
        }

        // get_param_category , is_type_parameter
        // three csv names : Data, Identity Data, Instance

        public BuiltInParameterGroup get_param_category( string param_name, out string csv_name)
        {
            string o = get_param_category_str(param_name);
       

            csv_name = o;
            
            // Example: Identity data maps to PG_IDENTITY_DATA, while Data, an unknown value or an
            // empty string all give PG_DATA.
            if (o.Equals("Data",StringComparison.CurrentCultureIgnoreCase) )
            {
                return BuiltInParameterGroup.PG_DATA;
            }
            else if (o.Equals("Identity Data", StringComparison.CurrentCultureIgnoreCase))
            {
                return BuiltInParameterGroup.PG_IDENTITY_DATA;
            }

            return BuiltInParameterGroup.PG_DATA;
        }


        public bool is_type_parameter(string param_name, out string csv_name)
        {
            string o = get_param_type_str(param_name);

            csv_name = o;

            // Only Type, in any case, makes a type parameter; Instance, blank values and missing
            // rules all return false.
            return o.Equals("Type", StringComparison.CurrentCultureIgnoreCase);

            
        }


        public bool try_parse_param_rules(string path)
        {
            rules.Clear();

            // The list is replaced by whatever Csv_Handler returns, so earlier rules do not
            // survive a reparse.
            bool ret = Csv_Handler.try_get_object_list(path, out rules);

            return ret;
        }
    }
}
