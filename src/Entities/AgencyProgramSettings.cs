/*
 * Links an agency, by id and code, to a program with a term, an enabled flag and timestamps.
 */
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

public class AgencyProgramSettings
{
	public int Id { get; set; }
	public int AgencyId { get; set; }
	public string? AgencyCode { get; set; }
	public int ProgramId { get; set; }
	public int Term { get; set; }
	public bool IsEnabled { get; set; }
	public DateTimeOffset DateCreated { get; set; }
	public DateTimeOffset LastModified { get; set; }
}
