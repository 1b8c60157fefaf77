VERSION 5.00
Begin {C62A69F0-16DC-11CE-9E98-00AA00574A4F} frmOrder
   Width = 240
   Height = 180
   Begin Forms.CommandButton CommandButton1
      Left = 12
      Top = 12
      Width = 72
      Height = 24
   End
   Begin Forms.Frame Frame1
      Left = 12
      Top = 48
      Width = 150
      Height = 60
      Begin Forms.TextBox TextBox1
         Left = 6
         Top = 6
         Width = 120
         Height = 18
      End
   End
End
Attribute VB_Name = "frmOrder"
Private Sub CommandButton1_Click()
    TextBox1.Text = "Ordered"
    CommandButton1.Enabled = False
End Sub
