/*
 * Class attribute whose Name replaces the default collection name, the type's full name, in
 * MongoUtil.
 */
using System;

namespace QuasaRio.Aliyun.Mongo
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MongoTableAttribute : Attribute
    {
		private string _name;
		public MongoTableAttribute(string name)
		{
			_name = name;
		}
		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}
    }
}
