/*
 * Declares a class-only attribute that stores one string, set through the constructor and readable
 * or writable via Name.
 */
using System;

namespace QuasaRio.Aliyun.Mongo.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MongoTableAttribute : Attribute
    {
        /// <summary>
        /// Shared by the constructor and the Name setter.
        /// </summary>
        private string _name;

        public MongoTableAttribute(string name)
        {
            this._name = name;
        }


        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
