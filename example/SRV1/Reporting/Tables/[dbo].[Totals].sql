CREATE TABLE [dbo].[Totals](
	[OrderId] [int] NOT NULL,
	[Total] [money] NOT NULL
) ON [PRIMARY]
GO
